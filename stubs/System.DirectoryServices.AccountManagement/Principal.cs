// Replacement for System.DirectoryServices.AccountManagement.Principal, written from the product's callers.
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A directory object (user or group). Built by the caller as a query example (Name set), or from a
    /// search result, in which case it holds the found entry.
    /// </summary>
    public abstract class Principal
    {
        /// <summary>Attributes read with each found principal.</summary>
        internal static readonly string[] LoadedProperties = { "cn", "member", "objectClass" };

        private DirectoryEntry entry;

        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        internal Principal(PrincipalContext context, SearchResult result) : this(context)
        {
            Path = result.Path;
            Name = Values(result, "cn").FirstOrDefault();
        }

        /// <summary>The attribute's values as text; none when the result lacks it (Mono's result then gives null for it).</summary>
        internal static List<string> Values(SearchResult result, string attribute)
        {
            List<string> values = new List<string>();
            if (result.Properties.Contains(attribute))
            {
                foreach (object value in result.Properties[attribute])
                {
                    values.Add(value.ToString());
                }
            }
            return values;
        }

        public PrincipalContext Context { get; }

        /// <summary>The object's name (its cn); in a query example it may hold * wildcards.</summary>
        public string Name { get; set; }

        /// <summary>LDAP URL of the found entry; null for a query example.</summary>
        internal string Path { get; }

        /// <summary>LDAP filter selecting the objects of this principal's kind.</summary>
        internal abstract string ClassFilter { get; }

        /// <summary>The found entry as a DirectoryEntry bound with the context's credentials; null for a query example.</summary>
        public object GetUnderlyingObject()
        {
            if (entry == null && Path != null)
            {
                entry = Context.CreateEntry(Path);
            }
            return entry;
        }
    }
}
