/*
 * Watches one user's Exchange folders and turns folder changes and due schedule slots into
 * PendingItem entries on the processor's shared PendingItemQueue. StartMonitoring builds
 * CrmSyncItems and folder monitors from the user's enabled sync settings and deploys categories.
 * Unless pulling is disabled, it then calls SubscribeToExchangeNotificationsImpl, and
 * IsMonitorActive records whether startup got that far. CheckPulls drains events from every
 * subscription in Pulls, matches each item event to the folder monitors kept in History, drops
 * stale or repeated events and enqueues the rest; CheckCrmItems enqueues due schedule entries.
 * After a pull failure, StopMonitoring and then StartMonitoring rebuild Pulls and CrmSyncItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using VALRABEX.Sync;
using VALRABEX.Sync.ClientServer;

namespace VALRABEX.Sync.Processor
{
    public partial class UserFolderMonitorExchange : UserFolderMonitor
    {
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Collects the subscriptions that threw during one CheckPulls call. It is cleared at the
        /// start of each call, and only its count is read: any entry forces a full restart.
        /// </summary>
        private PullSubscriptionList removeList = new PullSubscriptionList();

        /// <summary>
        /// Starts with empty lists and an inactive flag, so the first CheckPulls call goes through
        /// StartMonitoring.
        /// </summary>
        public UserFolderMonitorExchange()
            : base() {
            this.Pulls = new PullSubscriptionList();
            this.CrmSyncItems = new VALRABEX.Sync.Settings.ScheduledItemList();
            this.IsMonitorActive = false;
        }

        /// <summary>
        /// The as cast yields null when the active connection is not an ExchangeConnector; members
        /// that read this property then throw NullReferenceException.
        /// </summary>
        public ExchangeConnector ExchangeConnector {
            get {
                return this.User.ActiveConnection as ExchangeConnector;
            }
        }

        public bool IsGlobal {
            get { return this.ExchangeConnector.ExchangeVersion != ExchangeVersion.Exchange2007_SP1; }
        }

        /// <summary>
        /// Order matters: the flag becomes true before subscribing, so a failed subscription still
        /// leaves the monitor active and returns true. Failures in StartMonitoringImpl or in the
        /// logging around it land in the outer catch and return false.
        /// </summary>
        public override bool StartMonitoring()
        {
            try {
                StartMonitoringImpl();

                this.DeployUserCategories();

                this.IsMonitorActive = true;

                if (VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.ExchangePullingMode != VALRABEX.Sync.Settings.EAExchangePullingMode.Disabled) {
                    try {
                        SubscribeToExchangeNotificationsImpl();
                    } catch (Exception subscribeEx) {
                        // Only the Enabled mode reports a subscription failure; in any other
                        // non-Disabled mode the exception is swallowed without a log entry.
                        if (VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.ExchangePullingMode == VALRABEX.Sync.Settings.EAExchangePullingMode.Enabled) {
                            if (Settings.GlobalOptions.VerboseSynchronizer) {
                                log.Debug("error: failed to subscribe Exchange events: " + this.User.ExchangeUserId, subscribeEx);
                            } else {
                                log.Debug("error: failed to subscribe Exchange events: " + this.User.ExchangeUserId + "/" + subscribeEx.Message);
                            }

                            Client.NService.RegisterEvent(NotificationType.ExchangeConnectionFailed, this.User.ExchangeUserId + "/" + subscribeEx.Message);
                        }
                    }
                }
            } catch (Exception ex) {
                // Leaves the monitor inactive so the next CheckPulls retries startup. It also
                // reconnects when the connector is down and marks the shared options modified only
                // if that reconnect succeeds.
                this.IsMonitorActive = false;
                if (Settings.GlobalOptions.VerboseSynchronizer) {
                    log.Debug("error: failed to start folder monitoring: " + this.User.ExchangeUserId, ex);
                } else {
                    log.Debug("error: failed to start folder monitoring: " + this.User.ExchangeUserId + "/" + ex.Message);
                }

                Client.NService.RegisterEvent(NotificationType.ExchangeConnectionFailed, this.User.ExchangeUserId + "/" + ex.Message);

                if (!this.ExchangeConnector.IsConnected) {
                    this.ExchangeConnector.Connect();
                    if (Settings.GlobalOptions.VerboseSynchronizer) {
                        log.Debug("force re-connection to Exchange");
                    }
                    if (this.ExchangeConnector.IsConnected) {
                        VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.SetModified();
                    }
                }
            }
            return this.IsMonitorActive;
        }

        /// <summary>
        /// Appends to CrmSyncItems rather than replacing it, and only StopMonitoring empties it, so
        /// a restart must stop first. It also sets History, which CheckPulls and UnregisterMonitor
        /// depend on.
        /// </summary>
        public void StartMonitoringImpl() {
            // load history for CRM user
            this.History = this.Processor.History[this.User];

            // prepare list of folder monitors (CRM sync items)
            foreach (VALRABEX.Sync.Settings.SyncItemSetting syncItem in this.User.AllSyncSettings)
            {
                // A disabled setting gets neither a schedule entry nor a folder monitor.
                if (!syncItem.Enabled) {
                    log.Debug("Item disabled: " + syncItem.GetScope());
                    continue;
                }

                syncItem.ResolveFolder();
                // An unresolved folder produces two status messages, and the setting is skipped,
                // so it is never scheduled or monitored.
                if (syncItem.ResolvedFolder == null) {
                    this.Processor.OnStatus(string.Format(
                        VALRABEX.Common.Locale.Loc.S("$msgCreatingFolderForUser"),
                        syncItem.ExchangeFolder.Path.ToPath(),
                        this.User.ExchangeUserId));
                    // something bad happened
                    this.Processor.OnStatus("ERROR: Error creating folder");
                } else {
                    // lastUpdate starts at DateTime.MinValue and is then filled from the watermark
                    // stored under the setting's follow scope; it seeds the schedule entry's
                    // LastUpdate.
                    DateTime lastUpdate = DateTime.MinValue;
                    History.GetPullWatermark(syncItem.GetFollowScope(), User.ExchangeUserId, out lastUpdate);

                    var schedItem = new VALRABEX.Sync.Settings.ScheduledItem() {
                        SyncItem = syncItem,
                        ScheduleSettings = this.User.ExchangeSugarSyncSettings.SugarSchedule,
                        LastUpdate = lastUpdate
                    };

                    CrmSyncItems.Add(schedItem);

                    // Only E2S settings register a folder monitor keyed by the resolved folder's
                    // unique id, which is what lets pull events in that folder find this setting.
                    // Other directions get only the schedule entry.
                    if (syncItem.SyncDirection == VALRABEX.Sync.Settings.ExchangeSyncDirection.E2S) {
                        RegisterFolderMonitor(syncItem, syncItem.ResolvedFolder.Id.UniqueId);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when DeployOnStart is None. Each configured category goes to UpdateCategory
        /// with a flag that is true only for the All option, and the list is written back only if
        /// it reports Modified. Exceptions are logged and not rethrown, so category problems never
        /// stop StartMonitoring.
        /// </summary>
        public void DeployUserCategories() {
            if (VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.DeployCategories.DeployOnStart
                != VALRABEX.Sync.Settings.CategoryList.ExchangeCategoryDeployOptions.ExchangeCategoryDeployOnStartOptions.None)
            {
                try {
                    var masterCategoryList = VALRABEX.Sync.Settings.CategoryList.MasterCategoryList.Bind((this.User.ActiveConnection as ExchangeConnector).Service);

                    foreach (var cat in VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.DeployCategories.Categories)
                    {
                        masterCategoryList.UpdateCategory(new VALRABEX.Sync.Settings.CategoryList.Category(cat.Name, cat.Color, cat.Shortcut), VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.DeployCategories.DeployOnStart
                            == VALRABEX.Sync.Settings.CategoryList.ExchangeCategoryDeployOptions.ExchangeCategoryDeployOnStartOptions.All);
                    }

                    if (masterCategoryList.Modified) {
                        log.Debug("Deploying Categories into MCL: " + VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.DeployCategories.Categories);
                        masterCategoryList.Update();
                    }
                } catch (Exception ex) {
                    log.Debug("Error deploying categoris into MCL for user: " + User + ": " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Server-side subscriptions are cancelled only when one of the two unsubscribe flags is
        /// set; otherwise they are simply dropped locally. A failed Unsubscribe is logged and the
        /// loop moves on. History is not reset here.
        /// </summary>
        public override void StopMonitoring() {
            // unsubscribe
            foreach (PullSubscriptionInfo pull in this.Pulls) {
                if (FolderMonitor.UnsubscribeOnStopMinitoring || VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.UnsubscribeExchangeEventNotifications) {
                    try {
                        (pull.Subscription as PullSubscription).Unsubscribe();
                    } catch (Exception ex) {
                        log.Debug("Error unsubsribing " + pull.PullId + "/" + this.User.ExchangeUserId, ex);
                    }
                }
            }

            this.Pulls.Clear();
            this.CrmSyncItems.Clear();
            this.IsMonitorActive = false;
        }

        /// <summary>
        /// Delegates to the three-argument overload with an empty string as the last argument.
        /// </summary>
        public void RegisterFolderMonitor(VALRABEX.Sync.Settings.SyncItemSetting syncItem, string folder_id) {
            this.RegisterFolderMonitor(syncItem, folder_id, "");
        }

        /// <summary>
        /// Deletes the monitor record keyed by the user's Exchange id, the folder id and the sync
        /// id.
        /// </summary>
        public void UnregisterMonitor(string sugarUserId, string folder_id, string sync_id) {
            History.DeleteFolderMonitor(User.ExchangeUserId, folder_id, sync_id);
        }

        /// <summary>
        /// Returns at once when pulling is disabled. Otherwise it starts monitoring lazily and
        /// gives up for this call if startup fails.
        /// </summary>
        public override void CheckPulls()
        {
            if (VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.ExchangePullingMode == VALRABEX.Sync.Settings.EAExchangePullingMode.Disabled) {
                return;
            }

            if (!this.IsMonitorActive) {
                if (!this.StartMonitoring()) {
                    log.Debug("Pulling is not started for " + this.User.ExchangeUserId);
                    return;
                }
            }

            removeList.Clear();

            foreach (PullSubscriptionInfo pull in this.Pulls) {
                try {
                    // The counters and the unique-id map are per subscription and span all of its
                    // pages. The map keeps only the first event seen for each item id, so a later
                    // event for the same item in this call is skipped; the stored value 1 is only
                    // a marker.
                    int extraPageCount = 0;
                    int events = 0;
                    Dictionary<string, int> uniqueEventItems = new Dictionary<string, int>();

                    // there may be more pull events available, so we need to handle that
                    while (true) {
                        GetEventsResults events1 = (pull.Subscription as PullSubscription).GetEvents();
                        if (VALRABEX.Sync.Settings.GlobalOptions.VerboseEvents) {
                            log.Debug($"Exchange: pulling {events1.ItemEvents.Count()} item events. More events available: {(pull.Subscription as PullSubscription).MoreEventsAvailable}");
                        }
                        foreach (ItemEvent event1 in events1.ItemEvents) {
                            events++;
                            // Reports status once every 1000 events, for example at 1000 and 2000,
                            // with the timestamp of the event that reached the count.
                            if ((events % 1000) == 0) {
                                this.Processor.OnStatus("Pulling: " + events + " events, last: " + event1.TimeStamp);
                            }

                            if (VALRABEX.Sync.Settings.GlobalOptions.VerboseEvents) {
                                log.Debug("Checking event: " + event1.EventType + " OldItemId: " + (event1.OldItemId) + ": ItemId: " + event1.ItemId
                                    + " OldFolderId: " + event1.OldParentFolderId + " FolderId: " + event1.ParentFolderId);
                            }

                            // The duplicate check runs before the timestamp update, so
                            // pull.Timestamp ends up as the time of the last non-duplicate event.
                            if (uniqueEventItems.ContainsKey(event1.ItemId.UniqueId)) {
                                if (VALRABEX.Sync.Settings.GlobalOptions.VerboseEvents) {
                                    log.Debug("Exchange: duplicate item id in pull: " + event1.ItemId.UniqueId);
                                }
                                continue;
                            }
                            uniqueEventItems[event1.ItemId.UniqueId] = 1;

                            pull.Timestamp = event1.TimeStamp;
                            // Looks up the monitors of the event's current parent folder.
                            // monitorListNew keeps that same result so it can be merged back in
                            // after a move.
                            SQLiteHistoryAdapter.FoundFolderMoinitorList monitorList = this.History.FindFolderMonitor(this.User.ExchangeUserId, (event1 as NotificationEvent).ParentFolderId.UniqueId);
                            SQLiteHistoryAdapter.FoundFolderMoinitorList monitorListNew = monitorList;
                            // For a move that carries both old and new ids, each monitor of the
                            // old folder moves the history pair of the old item id to the new item
                            // id, with the same modification and sync times, so the linked CRM
                            // item stays paired. A monitor whose template does not come from the
                            // Exchange adapter gets its sync_id overwritten with "skipme" and is
                            // not re-paired.
                            if (event1.EventType == EventType.Moved && event1.OldItemId != null && (event1 as NotificationEvent).OldParentFolderId != null && event1.ItemId != null)
                            {
                                monitorList = this.History.FindFolderMonitor(this.User.ExchangeUserId, (event1 as NotificationEvent).OldParentFolderId.UniqueId);
                                foreach (var folderMon in monitorList) {
                                    var syncItem1 = User.FindSyncItemSetting(folderMon.sync_id);
                                    if (syncItem1 == null) {
                                        syncItem1 = User.FindSyncItemSettingOld(folderMon.sync_id);
                                    }
                                    if (syncItem1 != null) {
                                        DateTime lastModified = DateTime.MinValue;
                                        DateTime sync_time = DateTime.MinValue;
                                        string fromAdapter = "";
                                        string toAdapter = "";
                                        var template = syncItem1.GetTemplate();
                                        if (template.FromAdapter == "Exchange") {
                                            fromAdapter = template.FromModule;
                                            toAdapter = template.ToModule;
                                        } else {
                                            folderMon.sync_id = "skipme";
                                            continue;
                                        }
                                        var scope = syncItem1.GetScope();
                                        string localItemId = History.FindPairTyped(event1.OldItemId.UniqueId, fromAdapter, scope, toAdapter, ref lastModified, ref sync_time);

                                        if (!string.IsNullOrEmpty(event1.ItemId.UniqueId) && !string.IsNullOrEmpty(localItemId)) {
                                            this.History.RegisterPair(event1.ItemId.UniqueId, fromAdapter, lastModified, scope, localItemId, toAdapter, sync_time);
                                            if (VALRABEX.Sync.Settings.GlobalOptions.VerboseEvents) {
                                                log.Debug("Exchange item moved to folder with id: " + (event1 as NotificationEvent).ParentFolderId);
                                            }
                                        }
                                    }
                                }
                                // Adds the new folder's monitors to the old folder's list, so the
                                // loop below sees monitors from both folders. For any other event
                                // type, only the new folder's monitors are used.
                                monitorList.AddRange(monitorListNew);
                            }

                            if (VALRABEX.Sync.Settings.GlobalOptions.VerboseEvents && (monitorList.Count() == 0)) {
                                log.Debug("Exchange: folder monitor list is empty for " + this.User.ExchangeUserId + "/" + (event1 as NotificationEvent).ParentFolderId.UniqueId);
                            }
                            // for each SyncItemSetting
                            foreach (SQLiteHistoryAdapter.FoundFolderMonitor alert in monitorList) {
                                var syncItem = User.FindSyncItemSetting(alert.sync_id);
                                if (syncItem == null) {
                                    syncItem = User.FindSyncItemSettingOld(alert.sync_id);
                                }
                                if (syncItem != null) {
                                    // only check modification time in single moved or modified events
                                    if (event1.EventType == EventType.Modified || event1.EventType == EventType.Moved) {
                                        if (string.IsNullOrEmpty(alert.item_id))
                                        {
                                            DateTime lastModified = DateTime.MinValue;
                                            DateTime sync_time = DateTime.MinValue;
                                            string fromAdapter = "";
                                            string toAdapter = "";
                                            var template = syncItem.GetTemplate();
                                            if (template.FromAdapter == "Exchange") {
                                                fromAdapter = template.FromModule;
                                                toAdapter = template.ToModule;
                                            } else {
                                                toAdapter = template.FromModule;
                                                fromAdapter = template.ToModule;
                                            }
                                            var scope = syncItem.GetScope();
                                            // local item is not exist, check modification time
                                            var localItemId = History.FindPairTyped(event1.ItemId.UniqueId, fromAdapter, scope, toAdapter, ref lastModified, ref sync_time);
                                            if (VALRABEX.Sync.Settings.GlobalOptions.VerboseEvents) {
                                                log.Debug("Exchange: corresponding CRM item found: " + localItemId);
                                            }

                                            if (!string.IsNullOrEmpty(localItemId) && (event1.TimeStamp < lastModified)) {
                                                if (VALRABEX.Sync.Settings.GlobalOptions.VerboseEvents) {
                                                    log.DebugFormat("Exchange: skip modification event, known modtime: {0} timestamp: {1}", VALRABEX.Sync.Settings.GlobalOptions.MakeIsoDateTime(lastModified), VALRABEX.Sync.Settings.GlobalOptions.MakeIsoDateTime(event1.TimeStamp));
                                                }
                                                syncItem = null;
                                            }
                                        }
                                    }
                                }

                                // Drops settings that are disabled at the moment the event
                                // arrives, even if they were enabled when monitoring started.
                                if (syncItem != null && !syncItem.Enabled) {
                                    syncItem = null;
                                }

                                // FolderId is the event's current parent folder, Reason is the
                                // event type name and ParentItemId is the monitor's item_id.
                                // EnqueueUnique drops the entry if an identical one is already
                                // queued.
                                if (syncItem != null) {
                                    var evt2 = new PendingItem() {
                                        FolderId = (event1 as NotificationEvent).ParentFolderId.UniqueId,
                                        Reason = event1.EventType.ToString(),
                                        SyncItemSetting = syncItem,
                                        ItemId = event1.ItemId.UniqueId,
                                        ParentItemId = alert.item_id
                                    };

                                    this.Processor.PendingItemQueue.EnqueueUnique(evt2);
                                } else {
                                    if (VALRABEX.Sync.Settings.GlobalOptions.VerboseEvents) {
                                        log.Debug("Exchange: resolvedSyncItemSetting not found for " + alert.sync_id);
                                    }
                                }
                            }
                        }

                        // The watermark is saved to History with the last event timestamp after
                        // each page, and only when it changed, so a page that later throws does
                        // not roll back the pages already saved.
                        if (pull.Watermark != (pull.Subscription as PullSubscription).Watermark) {
                            // update history
                            pull.Watermark = (pull.Subscription as PullSubscription).Watermark;
                            this.History.SetPullWatermark(pull.PullId, this.User.ExchangeUserId, pull.Watermark, pull.Timestamp);
                        }

                        // Keeps paging while more events are available, up to MaxPullRetryCount
                        // extra pages; -1 removes the limit. With a limit of 3, pages one to four
                        // are processed and the counter reaches 4 after the fourth, which ends the
                        // loop. Any remaining events are left for a later call.
                        if ((pull.Subscription as PullSubscription).MoreEventsAvailable == true) {
                            if (++extraPageCount > FolderMonitor.MaxPullRetryCount && FolderMonitor.MaxPullRetryCount != -1) {
                                break;
                            }
                        } else {
                            break;
                        }
                    }
                } catch (Exception ex) {
                    log.Debug("Error pulling " + pull.PullId + "/" + this.User.ExchangeUserId, ex);
                    removeList.Add(pull);
                }
            }

            // A single failed subscription restarts everything: StopMonitoring clears Pulls and
            // CrmSyncItems, and StartMonitoring rebuilds them.
            if (removeList.Count > 0) {
                // the pulling must be restarted. Try reinit pulling
                this.StopMonitoring();
                this.StartMonitoring();
            }
        }

        /// <summary>
        /// Every entry here has a resolved folder, because StartMonitoringImpl adds only settings
        /// whose folder resolved. LastUpdate is stamped with the local time before enqueueing. The
        /// "Ready" item carries no ItemId, so EnqueueUnique suppresses a second one for the same
        /// setting and folder while the first is still queued.
        /// </summary>
        public override void CheckCrmItems() {
            foreach (VALRABEX.Sync.Settings.ScheduledItem crmItem in this.CrmSyncItems) {
                if (crmItem.IsReady()) {
                    crmItem.LastUpdate = DateTime.Now;

                    var evt2 = new PendingItem() {
                        FolderId = crmItem.SyncItem.ResolvedFolder.Id.UniqueId,
                        Reason = "Ready",
                        SyncItemSetting = crmItem.SyncItem
                    };

                    this.Processor.PendingItemQueue.EnqueueUnique(evt2);
                }
            }
        }

    }
}
