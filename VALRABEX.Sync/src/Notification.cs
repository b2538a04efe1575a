using System;

namespace VALRABEX.Sync
{
    /// <summary>
    /// One notice: queued for mail and the event log, cached for the monitor and sent to the
    /// journal viewer, so it is serializable.
    /// </summary>
    [Serializable]
    public class Notification
    {
        public NotificationType Type { get; set; }

        public NotificationEntryType EntryType { get; set; }

        public DateTime Timestamp { get; set; }

        public string Message { get; set; }

        public string ProfileName { get; set; }

        /// <summary>
        /// One tooltip line, e.g. "2024-01-02 10:00:00 Sales: SyncError: text", ended by a line break.
        /// </summary>
        public override string ToString()
        {
            return Timestamp.ToString("yyyy-MM-dd HH:mm:ss") + " " + ProfileName + ": " + Type + ": " + Message + Environment.NewLine;
        }
    }
}
