using System;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Kind of notice; each has its own e-mail template "&lt;name&gt;.tpl". A bit each, so
    /// GlobalOptions.SmtpNotificationFilter can hold any set of them.
    /// </summary>
    [Flags]
    public enum NotificationType
    {
        ServiceStart = 1,
        ServiceStop = 2,
        AgentInitialized = 4,
        AgentFinalized = 8,
        DailySummary = 16,
        SyncError = 32,
        FatalErrors = 64,
        Log = 128,
        LicenseExpiration = 256,
        LicenseNotFound = 512,
        CrmConnectionFailed = 1024,
        ExchangeConnectionFailed = 2048
    }
}
