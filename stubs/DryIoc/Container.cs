// Stand-in for the DryIoc container: registration of implementations (optionally keyed, singleton
// or transient) and of instances, resolution by constructor injection including IEnumerable<T> of
// every registration of T, and disposal of the singletons it created.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public interface IReuse
    {
    }

    public static class Reuse
    {
        public static readonly IReuse Transient = new ReuseKind();
        public static readonly IReuse Singleton = new ReuseKind();

        private sealed class ReuseKind : IReuse
        {
        }
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message)
        {
        }
    }

    public class Container : IDisposable
    {
        private readonly object syncRoot = new object();
        private readonly List<Registration> registrations = new List<Registration>();
        private readonly List<object> created = new List<object>();
        private bool disposed;

        public void Register<TService, TImplementation>(IReuse reuse = null, object serviceKey = null)
            where TImplementation : TService
        {
            this.Add(new Registration(typeof(TService), serviceKey) { ImplementationType = typeof(TImplementation), Reuse = reuse ?? Reuse.Transient });
        }

        public void RegisterInstance<TService>(TService instance)
        {
            this.Add(new Registration(typeof(TService), null) { Instance = instance, Reuse = Reuse.Singleton });
        }

        public TService Resolve<TService>()
        {
            return (TService)this.Resolve(typeof(TService), null);
        }

        public void Dispose()
        {
            List<object> instances;
            lock (this.syncRoot)
            {
                if (this.disposed)
                {
                    return;
                }

                this.disposed = true;
                instances = this.created.ToList();
                this.created.Clear();
            }

            // Disposed in reverse creation order, so a service goes before what it depends on.
            for (var i = instances.Count - 1; i >= 0; i--)
            {
                (instances[i] as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// DryIoc by default keeps both registrations of a service registered twice without a key,
        /// and resolving that service alone then fails; this stub keeps only the later one.
        /// </summary>
        private void Add(Registration registration)
        {
            lock (this.syncRoot)
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException(nameof(Container));
                }

                // A second registration of the same service and key replaces the first.
                this.registrations.RemoveAll(r => r.ServiceType == registration.ServiceType && Equals(r.ServiceKey, registration.ServiceKey));
                this.registrations.Add(registration);
            }
        }

        private object Resolve(Type serviceType, object serviceKey)
        {
            lock (this.syncRoot)
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException(nameof(Container));
                }

                return this.Resolve(serviceType, serviceKey, new Stack<Type>());
            }
        }

        private object Resolve(Type serviceType, object serviceKey, Stack<Type> path)
        {
            var registration = this.registrations.FirstOrDefault(r => r.ServiceType == serviceType && Equals(r.ServiceKey, serviceKey));
            if (registration != null)
            {
                return this.GetInstance(registration, path);
            }

            if (serviceKey == null && serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                // Every registration of the item type, keyed or not, in registration order.
                var itemType = serviceType.GetGenericArguments()[0];
                var items = this.registrations.Where(r => r.ServiceType == itemType).Select(r => this.GetInstance(r, path)).ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }

            throw new ContainerException($"Unable to resolve {serviceType.FullName}" + (serviceKey == null ? string.Empty : $" with service key {serviceKey}") +
                (path.Count == 0 ? string.Empty : " as dependency of " + string.Join(" <- ", path.Select(t => t.Name))));
        }

        private object GetInstance(Registration registration, Stack<Type> path)
        {
            if (registration.Instance != null)
            {
                return registration.Instance;
            }

            var type = registration.ImplementationType;
            if (path.Contains(type))
            {
                throw new ContainerException("Recursive dependency detected: " + string.Join(" <- ", path.Select(t => t.Name)) + " <- " + type.Name);
            }

            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
            if (constructors.Length != 1)
            {
                throw new ContainerException($"{type.FullName} must have exactly one public constructor, it has {constructors.Length}");
            }

            path.Push(type);
            var arguments = constructors[0].GetParameters().Select(p => this.Resolve(p.ParameterType, null, path)).ToArray();
            path.Pop();

            var instance = constructors[0].Invoke(arguments);
            if (registration.Reuse == Reuse.Singleton)
            {
                registration.Instance = instance;
            }

            if (registration.Reuse == Reuse.Singleton || instance is IDisposable)
            {
                this.created.Add(instance);
            }

            return instance;
        }

        private sealed class Registration
        {
            public Registration(Type serviceType, object serviceKey)
            {
                this.ServiceType = serviceType;
                this.ServiceKey = serviceKey;
            }

            public Type ServiceType { get; }

            public object ServiceKey { get; }

            public Type ImplementationType { get; set; }

            public IReuse Reuse { get; set; }

            public object Instance { get; set; }
        }
    }
}
