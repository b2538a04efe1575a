// Replacement for System.DirectoryServices.AccountManagement.UserPrincipal, written from the product's callers.
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>A user: a person entry (inetOrgPerson and the Active Directory user class derive from person), not a computer.</summary>
    public class UserPrincipal : Principal
    {
        /// <summary>
        /// Selects persons; Active Directory computers (also persons) are told apart afterwards by their
        /// object classes, because a filter naming a class the server lacks (computer, on OpenLDAP) is
        /// undefined and its negation would match nothing.
        /// </summary>
        internal const string Filter = "(objectClass=person)";

        internal UserPrincipal(PrincipalContext context, SearchResult result) : base(context, result)
        {
        }

        internal override string ClassFilter
        {
            get { return Filter; }
        }

        internal static bool IsUser(SearchResult result)
        {
            return !Values(result, "objectClass").Contains("computer", StringComparer.OrdinalIgnoreCase);
        }
    }
}
