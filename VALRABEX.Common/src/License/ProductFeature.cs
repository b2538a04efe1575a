/*
 * Product features as plain enum values, numbered from zero upward.
 */
namespace VALRABEX.Common.License
{
    public enum ProductFeature
    {
        PFConnection,
        Sync,
        CanSugar
    }
}
