// Replacement for Funq (the container of ServiceStack v3), written from the product's callers.
using System;
using System.Collections.Generic;

namespace Funq
{
    /// <summary>Holds service instances registered by the host's Configure.</summary>
    public class Container
    {
        readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public void Register<TService>(TService instance)
        {
            lock (instances)
                instances[typeof(TService)] = instance;
        }

        internal object TryResolve(Type type)
        {
            lock (instances)
                return instances.TryGetValue(type, out object instance) ? instance : null;
        }
    }
}
