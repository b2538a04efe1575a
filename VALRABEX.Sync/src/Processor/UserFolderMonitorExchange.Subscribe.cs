using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace VALRABEX.Sync.Processor
{
    public partial class UserFolderMonitorExchange
    {
        /// <summary>
        /// Minutes the server keeps an unread pull subscription.
        /// </summary>
        public static int PullSubscriptionTimeout = 30;

        private readonly List<string> monitoredFolders = new List<string>();

        /// <summary>
        /// Pull subscriptions and their watermarks are kept per mailbox.
        /// </summary>
        private string PullId {
            get { return this.User.ExchangeUserId; }
        }

        /// <summary>
        /// Records that events of the folder concern the sync item, so CheckPulls finds it.
        /// </summary>
        public override void RegisterFolderMonitor(VALRABEX.Sync.Settings.SyncItemSetting syncItem, string folder_id, string item_id) {
            this.History.RegisterFolderMonitor(PullId, this.User.ExchangeUserId, folder_id, syncItem.GetFollowScope(), item_id);
            if (!monitoredFolders.Contains(folder_id)) {
                monitoredFolders.Add(folder_id);
            }
        }

        /// <summary>
        /// One pull subscription on the user's monitored folders, resuming at the stored
        /// watermark, so events since the last pull are not lost.
        /// </summary>
        public void SubscribeToExchangeNotificationsImpl() {
            if (monitoredFolders.Count == 0) {
                return;
            }
            System.DateTime lastPull;
            string watermark = this.History.GetPullWatermark(PullId, this.User.ExchangeUserId, out lastPull);
            List<FolderId> folders = monitoredFolders.ConvertAll(id => new FolderId(id));
            PullSubscription subscription = this.ExchangeConnector.Service.SubscribeToPullNotifications(folders, PullSubscriptionTimeout,
                string.IsNullOrEmpty(watermark) ? null : watermark,
                EventType.Created, EventType.Modified, EventType.Moved, EventType.Deleted, EventType.Copied);
            this.Pulls.Add(new PullSubscriptionInfo() {
                Subscription = subscription,
                PullId = PullId,
                Watermark = subscription.Watermark,
                Timestamp = lastPull
            });
        }
    }
}
