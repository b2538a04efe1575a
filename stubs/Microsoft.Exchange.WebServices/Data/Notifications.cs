// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): pull subscriptions over the mailbox's event log.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class NotificationEvent
    {
        public EventType EventType { get; internal set; }
        public DateTime TimeStamp { get; internal set; }
        public FolderId ParentFolderId { get; internal set; }
        public FolderId OldParentFolderId { get; internal set; }
    }

    public sealed class ItemEvent : NotificationEvent
    {
        public ItemId ItemId { get; internal set; }
        public ItemId OldItemId { get; internal set; }
    }

    public sealed class FolderEvent : NotificationEvent
    {
        public FolderId FolderId { get; internal set; }
        public FolderId OldFolderId { get; internal set; }
        public int? UnreadCount { get; internal set; }
    }

    public sealed class GetEventsResults
    {
        internal GetEventsResults(IList<NotificationEvent> events) { AllEvents = new Collection<NotificationEvent>(events); }

        public Collection<NotificationEvent> AllEvents { get; private set; }
        public IEnumerable<ItemEvent> ItemEvents { get { return AllEvents.OfType<ItemEvent>(); } }
        public IEnumerable<FolderEvent> FolderEvents { get { return AllEvents.OfType<FolderEvent>(); } }
    }

    public abstract class SubscriptionBase
    {
        public string Id { get; internal set; }
        public string Watermark { get; internal set; }
        public ExchangeService Service { get; internal set; }
    }

    /// <summary>
    /// A pull subscription: each GetEvents returns the next events of the mailbox's log after the watermark
    /// that concern the subscribed folders. The watermark is the log's sequence number.
    /// </summary>
    public sealed class PullSubscription : SubscriptionBase
    {
        const int BatchSize = 100;
        readonly HashSet<string> folderIds;
        readonly HashSet<EventType> eventTypes;
        readonly int timeoutMinutes;
        DateTime lastPoll = DateTime.UtcNow;
        bool unsubscribed;

        internal PullSubscription(ExchangeService service, IEnumerable<string> folderIds, int timeout, string watermark, EventType[] eventTypes, StoreMailbox box)
        {
            if (timeout < 1 || timeout > 1440)
                throw new ArgumentOutOfRangeException("timeout", "The timeout must be between 1 and 1440 minutes.");
            Service = service;
            Id = Store.NewId();
            this.folderIds = folderIds == null ? null : new HashSet<string>(folderIds);
            this.eventTypes = new HashSet<EventType>(eventTypes ?? new EventType[0]);
            timeoutMinutes = timeout;
            long last = box.LastSeq(), seq;
            if (string.IsNullOrEmpty(watermark)) seq = last;
            else if (!long.TryParse(watermark, NumberStyles.None, CultureInfo.InvariantCulture, out seq) || seq > last)
                throw new ServiceResponseException(ServiceError.ErrorInvalidWatermark, "The watermark used for creating this subscription was not recognized.");
            Watermark = seq.ToString(CultureInfo.InvariantCulture);
        }

        public bool? MoreEventsAvailable { get; private set; }

        public GetEventsResults GetEvents()
        {
            var box = Service.Mailbox("GetEvents " + Id + " " + Watermark);
            if (unsubscribed)
                throw new ServiceResponseException(ServiceError.ErrorSubscriptionNotFound, "The specified subscription was not found.");
            if (DateTime.UtcNow - lastPoll > TimeSpan.FromMinutes(timeoutMinutes))
                throw new ServiceResponseException(ServiceError.ErrorExpiredSubscription, "The subscription has expired.");
            lastPoll = DateTime.UtcNow;
            long seq = long.Parse(Watermark, CultureInfo.InvariantCulture);
            var events = new List<NotificationEvent>();
            bool more = false;
            foreach (var e in box.EventsAfter(seq))
            {
                if (events.Count == BatchSize) { more = true; break; }
                seq = e.Seq;
                if (eventTypes.Count > 0 && !eventTypes.Contains(e.Type)) continue;
                if (folderIds != null && !folderIds.Contains(e.ParentId ?? "") && !folderIds.Contains(e.OldParentId ?? "")) continue;
                events.Add(ToEvent(e));
            }
            Watermark = seq.ToString(CultureInfo.InvariantCulture);
            MoreEventsAvailable = more;
            return new GetEventsResults(events);
        }

        static NotificationEvent ToEvent(StoreEvent e)
        {
            NotificationEvent n;
            // UnreadCount is never set on the FolderEvent built here, so it stays null, unlike the
            // EWS Managed API, where a Modified folder event carries the folder's new unread
            // count.
            if (e.IsFolder)
                n = new FolderEvent { FolderId = new FolderId(e.Id), OldFolderId = e.OldId == null ? null : new FolderId(e.OldId) };
            else
                n = new ItemEvent { ItemId = new ItemId(e.Id), OldItemId = e.OldId == null ? null : new ItemId(e.OldId) };
            n.EventType = e.Type;
            n.TimeStamp = Store.ToLocal(e.TimeUtc);
            n.ParentFolderId = e.ParentId == null ? null : new FolderId(e.ParentId);
            n.OldParentFolderId = e.OldParentId == null ? null : new FolderId(e.OldParentId);
            return n;
        }

        public void Unsubscribe()
        {
            Service.Mailbox("Unsubscribe " + Id);
            unsubscribed = true;
        }
    }
}
