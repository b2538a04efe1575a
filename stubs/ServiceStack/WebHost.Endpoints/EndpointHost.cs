// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ServiceStack.WebHost.Endpoints
{
    /// <summary>What the running host knows: its base path, routes, services and container (one host per process).</summary>
    internal static class EndpointHost
    {
        internal static string BasePath = "/";
        internal static Funq.Container Container = new Funq.Container();
        internal static readonly List<RestPath> RestPaths = new List<RestPath>();
        /// <summary>Request DTO type to the type of the service answering it.</summary>
        internal static readonly Dictionary<Type, Type> ServiceTypes = new Dictionary<Type, Type>();

        internal static void Load(IEnumerable<Assembly> assemblies)
        {
            RestPaths.Clear();
            ServiceTypes.Clear();
            foreach (Type type in assemblies.SelectMany(LoadableTypes))
            {
                foreach (RestServiceAttribute route in type.GetCustomAttributes(typeof(RestServiceAttribute), false))
                    RestPaths.Add(new RestPath(type, route.Path, route.Verbs));

                if (type.IsAbstract)
                    continue;
                // Only subclasses of ServiceBase<> are registered as services here, while
                // ServiceStack v3 also registers other IService implementations.
                for (Type t = type.BaseType; t != null; t = t.BaseType)
                {
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ServiceBase<>))
                    {
                        ServiceTypes[t.GetGenericArguments()[0]] = type;
                        break;
                    }
                }
            }
        }

        internal static Type FindRequestType(string name)
        {
            return ServiceTypes.Keys.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
