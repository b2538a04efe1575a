// Replacement for System.DirectoryServices.AccountManagement.GroupPrincipal, written from the product's callers.
using System.Collections.Generic;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>A group: an Active Directory group or an LDAP groupOfNames, whose member attribute holds the members' DNs.</summary>
    public class GroupPrincipal : Principal
    {
        internal const string Filter = "(|(objectClass=group)(objectClass=groupOfNames))";

        private readonly List<string> memberDns;

        public GroupPrincipal(PrincipalContext context) : base(context)
        {
            memberDns = new List<string>();
        }

        internal GroupPrincipal(PrincipalContext context, SearchResult result) : base(context, result)
        {
            memberDns = Values(result, "member");
        }

        internal override string ClassFilter
        {
            get { return Filter; }
        }

        /// <summary>
        /// The direct members, read one by one from the server: users as UserPrincipal, groups as
        /// GroupPrincipal (not expanded). Members of other classes, and DNs that name no entry (such as
        /// the placeholder member a groupOfNames must hold), are left out.
        /// </summary>
        public IEnumerable<Principal> Members
        {
            get
            {
                List<Principal> members = new List<Principal>();
                foreach (string dn in memberDns)
                {
                    SearchResult result = Context.FindEntry(Path, dn, UserPrincipal.Filter);
                    if (result != null && UserPrincipal.IsUser(result))
                    {
                        members.Add(new UserPrincipal(Context, result));
                        continue;
                    }
                    result = Context.FindEntry(Path, dn, GroupPrincipal.Filter);
                    if (result != null)
                    {
                        members.Add(new GroupPrincipal(Context, result));
                    }
                }
                return members;
            }
        }
    }
}
