// Replacement for System.DirectoryServices.AccountManagement.PrincipalContext, written from the product's callers.
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The directory the principals come from: an LDAP server (host or host:port, as the caller passes it)
    /// and the credentials to bind with. With no server, Mono's DirectoryEntry picks its configured
    /// default host and naming context. User names are bind names (a DN, or a UPN for Active Directory).
    /// </summary>
    public class PrincipalContext
    {
        public PrincipalContext(ContextType contextType) : this(contextType, null, null, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name) : this(contextType, name, null, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name, string userName, string password)
        {
            ContextType = contextType;
            Name = name;
            UserName = userName;
            Password = password;
        }

        public ContextType ContextType { get; }

        public string Name { get; }

        public string UserName { get; }

        internal string Password { get; }

        internal DirectoryEntry CreateEntry(string path)
        {
            return new DirectoryEntry(path, UserName, Password);
        }

        /// <summary>
        /// The entry searches start from: the server's default naming context (Active Directory), or
        /// else its first naming context (other LDAP servers), both read from the server's rootDSE (the
        /// entry with the empty DN; these operational attributes come only when asked for by name).
        /// </summary>
        internal DirectoryEntry GetSearchRoot()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return CreateEntry(null);
            }
            string baseDn;
            using (DirectoryEntry server = CreateEntry("LDAP://" + Name + "/"))
            using (DirectorySearcher rootDse = new DirectorySearcher(server, "(objectClass=*)", new[] { "defaultNamingContext", "namingContexts" }, SearchScope.Base))
            {
                SearchResult result = rootDse.FindOne();
                baseDn = Principal.Values(result, "defaultNamingContext").Concat(Principal.Values(result, "namingContexts")).FirstOrDefault();
            }
            return CreateEntry("LDAP://" + Name + "/" + baseDn);
        }

        /// <summary>
        /// Reads the entry with the given DN, on the server that an earlier result's path names, when it
        /// matches the filter; null when it does not, or when the DN names no entry.
        /// </summary>
        internal SearchResult FindEntry(string serverPath, string dn, string filter)
        {
            int hostStart = serverPath.IndexOf("://", StringComparison.Ordinal) + 3;
            int hostEnd = serverPath.IndexOf('/', hostStart);
            string server = hostEnd < 0 ? serverPath : serverPath.Substring(0, hostEnd);
            using (DirectoryEntry entry = CreateEntry(server + "/" + dn))
            using (DirectorySearcher searcher = new DirectorySearcher(entry, filter, Principal.LoadedProperties, SearchScope.Base))
            {
                try
                {
                    return searcher.FindOne();
                }
                catch (Exception x) when (IsNoSuchObject(x))
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Mono's DirectorySearcher reports a missing search base as its LDAP library's exception with
        /// result code 32 (noSuchObject); .NET as a DirectoryServicesCOMException with 0x80072030.
        /// </summary>
        private static bool IsNoSuchObject(Exception x)
        {
            if (x is DirectoryServicesCOMException com)
            {
                return com.ErrorCode == unchecked((int)0x80072030);
            }
            return Equals(x.GetType().GetProperty("ResultCode")?.GetValue(x), 32);
        }
    }
}
