// Replacement for System.DirectoryServices.AccountManagement.ContextType, written from the product's callers.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>Kind of store a PrincipalContext reaches; only a directory reached over LDAP is supported.</summary>
    public enum ContextType
    {
        Domain
    }
}
