namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Direction of a sync template. The name is written to the journal and parsed back from it.
    /// </summary>
    public enum ExchangeSyncDirection
    {
        /// <summary>No template, or the template sets no direction.</summary>
        Undefined,
        /// <summary>Not a template sync (for example archiving).</summary>
        None,
        /// <summary>Exchange to CRM.</summary>
        E2S,
        /// <summary>CRM to Exchange.</summary>
        S2E
    }
}
