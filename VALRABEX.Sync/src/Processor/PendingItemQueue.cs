/*
 * Holds pending sync work, logs each enqueue and can drop exact duplicates. Enqueue hides the base
 * method with new, so its logging runs only when it is called through a PendingItemQueue
 * reference; EnqueueUnique calls it that way.
 */
using System.Collections.Generic;
using log4net;
using VALRABEX.Sync.Settings;
using Microsoft.Exchange.WebServices.Data;
using VALRABEX.Sync.ClientServer;
using System.Collections;

namespace VALRABEX.Sync.Processor
{
    public class PendingItemQueue : Queue<PendingItem>
    {
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public new void Enqueue(PendingItem item) {
            if (Settings.GlobalOptions.VerboseCRM) {
                log.Debug("Enqueueing pending item: " + item);
            }
            base.Enqueue(item);
        }

        /// <summary>
        /// Scans every queued item, so the cost grows with queue length. The item is added only if
        /// no queued entry matches it on all five fields, with SyncItemSetting compared by ==.
        /// </summary>
        public void EnqueueUnique(PendingItem item) {
            bool found = false;
            foreach (PendingItem i in this)
            {
                if (i.ItemId == item.ItemId && i.FolderId == item.FolderId && i.ParentItemId == item.ParentItemId && i.Reason == item.Reason && i.SyncItemSetting == item.SyncItemSetting)
                {
                    found = true;
                }
            }

            if (!found) {
                log.DebugFormat("Exchange: processing event: {0}", item.ToString());
                this.Enqueue(item);
            } else {
                if (Settings.GlobalOptions.VerboseEvents) {
                    log.DebugFormat("Exchange: skipping duplicate event: {0}", item.ToString());
                }
            }
        }
    }
}
