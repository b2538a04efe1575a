namespace VALRABEX.Sync
{
    /// <summary>
    /// Severity of a notice, as shown in the journal viewer and the event log.
    /// </summary>
    public enum NotificationEntryType
    {
        Information,
        Warning,
        Error
    }
}
