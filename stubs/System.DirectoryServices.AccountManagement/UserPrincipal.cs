// Replacement for System.DirectoryServices.AccountManagement.UserPrincipal, written from the product's callers.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>A user: a person entry (inetOrgPerson and the Active Directory user class derive from person), not a computer.</summary>
    public class UserPrincipal : Principal
    {
        internal const string Filter = "(&(objectClass=person)(!(objectClass=computer)))";

        internal UserPrincipal(PrincipalContext context, SearchResult result) : base(context, result)
        {
        }

        internal override string ClassFilter
        {
            get { return Filter; }
        }
    }
}
