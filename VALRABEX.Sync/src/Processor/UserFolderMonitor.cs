/*
 * Base per-user monitor holding the processor, the user's settings, an activity flag, pull
 * subscriptions, scheduled CRM items and a history adapter. Every virtual operation is an empty
 * default, and StartMonitoring returns false, so real behaviour comes from overriding classes.
 */
namespace VALRABEX.Sync.Processor
{
    public class UserFolderMonitor
    {
        public SyncProcessor Processor { get; set; }

        public Settings.UserSyncSettings User { get; set; }

        /// <summary>
        /// FolderMonitor.StartAll reads this after StartMonitoring and treats false as a failed
        /// start.
        /// </summary>
        public bool IsMonitorActive { get; set; }

        public virtual bool StartMonitoring()
        {
            return false;
        }

        public virtual void StopMonitoring()
        {

        }

        public PullSubscriptionList Pulls { get; set; }

        public Settings.ScheduledItemList CrmSyncItems { get; set; }

        protected SQLiteHistoryAdapter History { get; set; }

        public virtual void CheckPulls()
        {

        }

        public virtual void CheckCrmItems()
        {

        }

        public virtual void RegisterFolderMonitor(Settings.SyncItemSetting syncItem, string folder_id, string item_id)
        {
            
        }
    }
}
