namespace VALRABEX.Sync
{
    /// <summary>
    /// Takes over a notice registered with NotificationService.RegisterEvent.
    /// </summary>
    public delegate void RegisterNotificationEventHandler(Notification n);
}
