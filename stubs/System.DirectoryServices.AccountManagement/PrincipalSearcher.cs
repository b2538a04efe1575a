// Replacement for System.DirectoryServices.AccountManagement.PrincipalSearcher, written from the product's callers.
using System.Collections.Generic;
using System.Text;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// Finds the principals like a query example: same kind, and the same name when the example has one
    /// (matched on the name attribute, which is the cn in LDAP schemas and the RDN value in Active Directory).
    /// </summary>
    public class PrincipalSearcher : IDisposable
    {
        public PrincipalSearcher(Principal queryFilter)
        {
            QueryFilter = queryFilter;
        }

        public Principal QueryFilter { get; set; }

        public PrincipalSearchResult<Principal> FindAll()
        {
            PrincipalContext context = QueryFilter.Context;
            string filter = QueryFilter.ClassFilter;
            if (!string.IsNullOrEmpty(QueryFilter.Name))
            {
                filter = "(&" + filter + "(name=" + EscapeValue(QueryFilter.Name) + "))";
            }
            List<Principal> found = new List<Principal>();
            using (DirectoryEntry root = context.GetSearchRoot())
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter, Principal.LoadedProperties, SearchScope.Subtree))
            {
                foreach (SearchResult result in searcher.FindAll())
                {
                    if (QueryFilter is GroupPrincipal)
                    {
                        found.Add(new GroupPrincipal(context, result));
                    }
                    else if (UserPrincipal.IsUser(result))
                    {
                        found.Add(new UserPrincipal(context, result));
                    }
                }
            }
            return new PrincipalSearchResult<Principal>(found);
        }

        /// <summary>Escapes a filter value (RFC 4515), keeping * as a wildcard.</summary>
        private static string EscapeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        public void Dispose()
        {
        }
    }
}
