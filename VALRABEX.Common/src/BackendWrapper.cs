namespace VALRABEX.Common
{
    /// <summary>
    /// Common base of the backends a tool context holds (the CRM and the mail system).
    /// </summary>
    public interface BackendWrapper
    {
    }
}
