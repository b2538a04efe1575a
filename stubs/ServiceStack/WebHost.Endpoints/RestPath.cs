// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceHost;

namespace ServiceStack.WebHost.Endpoints
{
    /// <summary>One [RestService] template: literal segments, {Name} variables and a trailing {Name*} for the rest.</summary>
    internal class RestPath : IRestPath
    {
        readonly string[] segments;
        readonly string[] verbs;

        internal RestPath(Type requestType, string path, string verbs)
        {
            RequestType = requestType;
            segments = Split(path);
            this.verbs = string.IsNullOrEmpty(verbs) ? null
                : verbs.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public Type RequestType { get; private set; }

        bool HasWildcard => segments.Length > 0 && IsVariable(segments[segments.Length - 1]) && segments[segments.Length - 1].EndsWith("*}");

        /// <summary>Returns -1 when the path does not match, else a score: more literal segments win, then no wildcard.</summary>
        internal int Match(string httpMethod, string pathInfo)
        {
            if (verbs != null && httpMethod != null && !verbs.Any(v => string.Equals(v, httpMethod, StringComparison.OrdinalIgnoreCase)))
                return -1;
            string[] parts = Split(pathInfo);
            if (HasWildcard ? parts.Length < segments.Length : parts.Length != segments.Length)
                return -1;
            int literals = 0;
            for (int i = 0; i < segments.Length; i++)
            {
                if (IsVariable(segments[i]))
                    continue;
                if (!string.Equals(segments[i], parts[i], StringComparison.OrdinalIgnoreCase))
                    return -1;
                literals++;
            }
            return literals * 2 + (HasWildcard ? 0 : 1);
        }

        /// <summary>Values of the template's variables in a matching path.</summary>
        internal Dictionary<string, string> GetVariables(string pathInfo)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string[] parts = Split(pathInfo);
            for (int i = 0; i < segments.Length && i < parts.Length; i++)
            {
                if (!IsVariable(segments[i]))
                    continue;
                string name = segments[i].Trim('{', '}', '*');
                bool rest = segments[i].EndsWith("*}");
                values[name] = rest ? string.Join("/", parts.Skip(i)) : parts[i];
            }
            return values;
        }

        static bool IsVariable(string segment) => segment.StartsWith("{") && segment.EndsWith("}");

        static string[] Split(string path) =>
            (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
    }
}
