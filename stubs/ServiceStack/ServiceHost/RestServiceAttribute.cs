// Replacement for ServiceStack v3, written from the product's callers.
using System;

namespace ServiceStack.ServiceHost
{
    /// <summary>Routes a request DTO type to a path template such as "/agent/{ClientId}/{Data*}".</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RestServiceAttribute : Attribute
    {
        public RestServiceAttribute(string path) : this(path, null) { }

        public RestServiceAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; private set; }

        /// <summary>Comma separated HTTP verbs; null for any.</summary>
        public string Verbs { get; private set; }
    }
}
