// Stand-in for XLabs.Ioc (package not served): a container that holds registered instances
// and the static Resolver the shared code asks for them.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public class SimpleContainer : IResolver
    {
        readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public SimpleContainer Register<T>(T instance) where T : class
        {
            instances[typeof(T)] = instance;
            return this;
        }

        public IResolver GetResolver()
        {
            return this;
        }

        public T Resolve<T>() where T : class
        {
            object instance;
            return instances.TryGetValue(typeof(T), out instance) ? (T)instance : null;
        }
    }

    public static class Resolver
    {
        static IResolver current;

        public static void SetResolver(IResolver resolver)
        {
            current = resolver;
        }

        public static T Resolve<T>() where T : class
        {
            if (current == null)
                throw new InvalidOperationException("No resolver set; call Resolver.SetResolver first.");
            return current.Resolve<T>();
        }
    }
}
