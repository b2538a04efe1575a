namespace VALRABEX.Sync
{
    /// <summary>
    /// Where a notice is delivered; the duplicate check keeps last-sent times per value.
    /// </summary>
    public enum NotificationProcessingType
    {
        Mail,
        EventLog
    }
}
