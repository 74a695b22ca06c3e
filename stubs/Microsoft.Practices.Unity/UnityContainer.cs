// Stands in for Microsoft.Practices.Unity (Unity 2): a small container that resolves registered instances,
// registered type mappings and unregistered concrete classes, filling the longest public constructor
// with resolved arguments. Written from the program's callers; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Unity
{
    public class ResolutionFailedException : Exception
    {
        public ResolutionFailedException(Type type, string message, Exception inner)
            : base("Resolution of the dependency failed, type = \"" + type + "\": " + message, inner)
        {
        }
    }

    /// <summary>How long a resolved object lives: a new one each time, or one per container.</summary>
    public abstract class LifetimeManager
    {
        internal object Value;
        internal abstract bool Keeps { get; }
    }

    public class TransientLifetimeManager : LifetimeManager
    {
        internal override bool Keeps { get { return false; } }
    }

    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        internal override bool Keeps { get { return true; } }
    }

    public interface IUnityContainer : IDisposable
    {
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager);
        IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime);
        object Resolve(Type t, string name);
        bool IsRegistered(Type t, string name);
    }

    public class UnityContainer : IUnityContainer
    {
        private sealed class Registration
        {
            public Type To;
            public LifetimeManager Lifetime;
        }

        private readonly Dictionary<Tuple<Type, string>, Registration> registrations = new Dictionary<Tuple<Type, string>, Registration>();
        public UnityContainer()
        {
            RegisterInstance(typeof(IUnityContainer), null, this, new ContainerControlledLifetimeManager());
        }

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager)
        {
            // Unity 2 rejects a LifetimeManager instance already used by another registration;
            // this stub accepts it, so both registrations share one kept value.
            registrations[Tuple.Create(from ?? to, name)] = new Registration { To = to ?? from, Lifetime = lifetimeManager ?? new TransientLifetimeManager() };
            return this;
        }

        public IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime)
        {
            var lm = lifetime ?? new ContainerControlledLifetimeManager();
            lm.Value = instance;
            registrations[Tuple.Create(t, name)] = new Registration { To = instance.GetType(), Lifetime = lm };
            return this;
        }

        public bool IsRegistered(Type t, string name)
        {
            return Find(t, name) != null;
        }

        private Registration Find(Type t, string name)
        {
            Registration r;
            return registrations.TryGetValue(Tuple.Create(t, name), out r) ? r : null;
        }

        public object Resolve(Type t, string name)
        {
            try
            {
                return Build(t, name, new Stack<Type>());
            }
            catch (ResolutionFailedException) { throw; }
            catch (Exception ex)
            {
                throw new ResolutionFailedException(t, ex.Message, ex);
            }
        }

        private object Build(Type t, string name, Stack<Type> building)
        {
            Registration r = Find(t, name);
            if (r != null && r.Lifetime.Keeps && r.Lifetime.Value != null) return r.Lifetime.Value;
            Type concrete = r != null ? r.To : t;
            if (concrete.IsInterface || concrete.IsAbstract)
                throw new ResolutionFailedException(t, "the type is an interface or abstract class and has no registered mapping", null);
            // Unity 2 does not check for circular constructor dependencies, so such a chain
            // overflows the stack there; this stub throws ResolutionFailedException instead.
            if (building.Contains(concrete))
                throw new ResolutionFailedException(t, "circular constructor dependency", null);
            building.Push(concrete);
            // Unity 2 takes a constructor marked [InjectionConstructor] first and throws when two
            // constructors share the longest parameter list; this stub ignores the attribute,
            // takes whichever comes first, and injects no properties or methods.
            ConstructorInfo ctor = concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null)
                throw new ResolutionFailedException(t, "the type has no public constructor", null);
            object[] args = ctor.GetParameters().Select(p => Build(p.ParameterType, null, building)).ToArray();
            object result = ctor.Invoke(args);
            building.Pop();
            if (r != null && r.Lifetime.Keeps) r.Lifetime.Value = result;
            return result;
        }

        public void Dispose()
        {
            foreach (var r in registrations.Values)
                if (r.Lifetime.Keeps && !ReferenceEquals(r.Lifetime.Value, this) && r.Lifetime.Value is IDisposable)
                    ((IDisposable)r.Lifetime.Value).Dispose();
            registrations.Clear();
        }
    }

    /// <summary>The generic shorthands of Unity's container extensions.</summary>
    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), null, null);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManager lifetimeManager) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeManager);
        }

        public static IUnityContainer RegisterType(this IUnityContainer container, Type from, Type to, LifetimeManager lifetimeManager)
        {
            return container.RegisterType(from, to, null, lifetimeManager);
        }

        public static IUnityContainer RegisterInstance<T>(this IUnityContainer container, T instance)
        {
            return container.RegisterInstance(typeof(T), null, instance, null);
        }

        public static T Resolve<T>(this IUnityContainer container)
        {
            return (T)container.Resolve(typeof(T), null);
        }

        public static object Resolve(this IUnityContainer container, Type t)
        {
            return container.Resolve(t, null);
        }
    }
}
