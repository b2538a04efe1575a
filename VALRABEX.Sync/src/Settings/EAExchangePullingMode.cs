namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// How Exchange changes are pulled through event subscriptions.
    /// </summary>
    public enum EAExchangePullingMode
    {
        /// <summary>No subscriptions; folders sync on schedule only.</summary>
        Disabled,
        /// <summary>Subscribe; a failed subscription is reported.</summary>
        Enabled,
        /// <summary>Subscribe; a failed subscription is not reported (the default).</summary>
        Strict
    }
}
